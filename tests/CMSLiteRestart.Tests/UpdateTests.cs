using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace CMSLiteRestart.Tests
{
    // Starts CMSLiteRestart.exe as the README does, from an install's VMS folder, against Debian's pyftpdlib on 127.0.0.1.
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test has its own tree, removed in
        /// Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "CMSLiteRestartTests_" + Guid.NewGuid().ToString("N"));
        readonly int port;
        Process server;

        public UpdateTests()
        {
            // Binding port 0 lets the system choose a free port. It is released so the FTP server
            // can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The server's files are dated 2020: newer than the 2001 local copy, older than the
            // 2030 ones.
            Write("srv/VMS/a.txt", "new a", 2020);
            Write("srv/VMS/Record_CMS_4/b.txt", "new b", 2020);
            // tmp becomes the program's TMPDIR, so its working folder lies inside dir and is
            // deleted with it.
            Directory.CreateDirectory(Path.Combine(dir, "tmp"));
            // The assembly holding FTPClient is the program under test. It is copied in as the
            // installed exe with its own config.
            string exe = typeof(FTPClient).Assembly.Location;
            Directory.CreateDirectory(Path.Combine(dir, "inst/VMS"));
            File.Copy(exe, Path.Combine(dir, "inst/VMS/CMSLiteRestart.exe"));
            File.WriteAllText(Path.Combine(dir, "inst/VMS/CMSLiteRestart.exe.config"), "<configuration><appSettings>"
                + "<add key=\"FTPIP\" value=\"127.0.0.1\" /><add key=\"FTPPort\" value=\"" + port + "\" />"
                + "<add key=\"FTPUser\" value=\"anonymous\" /><add key=\"FTPPassword\" value=\"\" /></appSettings></configuration>");
        }

        void Write(string path, string text, int year)
        {
            string file = Path.Combine(dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            File.SetLastWriteTime(file, new DateTime(year, 1, 1));
        }

        void StartServer()
        {
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + port + " -d \"" + Path.Combine(dir, "srv") + "\"")
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Waits up to 100 × 100 ms = 10 s, returning on the first accepted connection. If none
            // is accepted, it returns anyway and the run's assertions report it.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        void RunProgram()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "inst/VMS/CMSLiteRestart.exe") + "\"") { UseShellExecute = false };
            // MONO_IOMAP=all has Mono accept backslashes and any case in paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(dir, "tmp");
            using (Process p = Process.Start(start))
            {
                // A run that hangs fails after 60 s instead of blocking the suite.
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        string Snapshot()
        {
            // The served files are left out. Every other file is listed with its path,
            // modification ticks and content hash. String hashes agree within one process, and
            // both snapshots are taken in the same test.
            return string.Join("\n", Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.Contains("/srv/")).OrderBy(f => f)
                .Select(f => f + " " + File.GetLastWriteTime(f).Ticks + " " + File.ReadAllText(f).GetHashCode()));
        }

        [Fact]
        public void DownloadsTheNewerAndTheMissingFileAndMovesThemIntoPlace()
        {
            Write("inst/VMS/a.txt", "old a", 2001);
            StartServer();
            RunProgram();

            Assert.Equal("new a", File.ReadAllText(Path.Combine(dir, "inst/VMS/a.txt")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(dir, "inst/VMS/Record_CMS_4/b.txt")));
            // The file keeps the server's date rather than the time it was downloaded.
            Assert.Equal(2020, File.GetLastWriteTime(Path.Combine(dir, "inst/VMS/Record_CMS_4/b.txt")).Year);
            Assert.False(File.Exists(Path.Combine(dir, "inst/VMS/updateF.txt")));
            Assert.False(Directory.Exists(Path.Combine(dir, "tmp/MELBETRALiteNewer")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChangesNothingWhenNothingIsNewerOrTheServerIsDown(bool serverUp)
        {
            // Local files dated 2030 are newer than the server's, so a running server gives
            // nothing to fetch.
            Write("inst/VMS/a.txt", "local a", 2030);
            Write("inst/VMS/Record_CMS_4/b.txt", "local b", 2030);
            if (serverUp) StartServer();
            string before = Snapshot();
            RunProgram();
            Assert.Equal(before, Snapshot());
        }

        public void Dispose()
        {
            // The server is stopped and waited for before its folder is deleted.
            if (server != null) { server.Kill(); server.WaitForExit(); }
            Directory.Delete(dir, true);
        }
    }
}
