using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using QRecord_sd;
using Xunit;

namespace QRecord.Tests
{
    /// <summary>
    /// The camera stand-in (Camera.exe) on a free port, with its settings; the lines it writes.
    /// </summary>
    public sealed class CameraProcess : IDisposable
    {
        /// <summary>
        /// Filled by the reader thread below and drained with TryTake, so each line is handed out
        /// only once.
        /// </summary>
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        public readonly int Port;
        private readonly Process m_Process;

        public CameraProcess(string settings)
        {
            // The camera's standard output is redirected so that the port it reports can be read
            // from it.
            m_Process = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Camera.exe"), "0 " + settings) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reads until the stream closes. As a background thread it cannot keep the test host
            // alive after the camera is killed.
            new Thread(() => { string read; while ((read = m_Process.StandardOutput.ReadLine()) != null) Lines.Add(read); }) { IsBackground = true }.Start();
            string line;
            // The first line must come within 60 s, or the test fails here.
            Assert.True(Lines.TryTake(out line, 60000));
            // The first line ends in ':' followed by the port. For example, "...:5541" gives 5541.
            Port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
        }

        public string Url(string path, string password = "pw")
        {
            // The default "pw" matches the Password=pw setting the tests give the camera. Pass
            // another password to be refused.
            return "rtsp://admin:" + password + "@127.0.0.1:" + Port + path;
        }

        public void Dispose()
        {
            // Killed, not asked to stop, and not waited for.
            m_Process.Kill();
            m_Process.Dispose();
        }
    }

    /// <summary>
    /// QRecord_sd.exe started as the supervisor starts it ("url base64-of-the-XML-param" as one argument); the status
    /// messages it writes, decoded.
    /// </summary>
    public sealed class RecorderProcess : IDisposable
    {
        /// <summary>
        /// Written by the reader thread and read by the test thread, so every access takes the
        /// lock.
        /// </summary>
        public readonly List<CQMessgae> Messages = new List<CQMessgae>();
        private readonly Process m_Process;

        public RecorderProcess(CQRecordParam param)
        {
            string base64;
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    // The writer's using block closes it, which flushes the XML into the stream
                    // before ToArray copies it.
                    new XmlSerializer(typeof(CQRecordParam)).Serialize(writer, param);
                }
                base64 = Convert.ToBase64String(stream.ToArray());
            }
            m_Process = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QRecord_sd.exe"), "\"" + param.Url + " " + base64 + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            XmlSerializer xml = new XmlSerializer(typeof(CQMessgae));
            // Each output line is one base64 CQMessgae, kept in arrival order.
            new Thread(() =>
            {
                string read;
                while ((read = m_Process.StandardOutput.ReadLine()) != null)
                {
                    CQMessgae msg = (CQMessgae)xml.Deserialize(new MemoryStream(Convert.FromBase64String(read)));
                    lock (Messages) Messages.Add(msg);
                }
            }) { IsBackground = true }.Start();
        }

        public static CQRecordParam Param(string url, string dir)
        {
            return new CQRecordParam()
            {
                Url = url,
                UseRTCP = true,
                CameraFolder = dir,
                StreamFolder = Path.Combine(dir, "101"),
                PreviewSnaphshotFolder = Path.Combine(dir, "PreviewSnapshot"),
                PlayFileManagerDBName = Path.Combine(dir, "PlayFileManger.db"),
                StreamKey = 101,
                MaxSize_PlayFile = 1,
                TimeOut = 20
            };
        }

        public void Send(string line)
        {
            m_Process.StandardInput.WriteLine(line);
            m_Process.StandardInput.Flush();
        }

        public void Send(CQRecordCommand command)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    new XmlSerializer(typeof(CQRecordCommand)).Serialize(writer, command);
                }
                Send(Convert.ToBase64String(stream.ToArray()));
            }
        }

        /// <summary>
        /// Sends X and waits for the recorder to end; its messages then.
        /// </summary>
        public List<CQMessgae> Exit()
        {
            Send("X");
            Assert.True(m_Process.WaitForExit(60000), "the recorder did not end");
            // The reader thread can still be adding the last lines after the process has exited.
            // The pause gives it time before the copy.
            Thread.Sleep(200);
            // A copy, so the caller's list no longer changes.
            lock (Messages) return Messages.ToList();
        }

        /// <summary>
        /// Polls every 50 ms for up to 60 s. A matching message that arrived earlier also counts.
        /// </summary>
        public void WaitFor(RecordStates state)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 60000)
            {
                lock (Messages)
                {
                    if (Messages.Any(x => x.State == state)) return;
                }
                Thread.Sleep(50);
            }
            Assert.Fail("no " + state + " message");
        }

        public void Dispose()
        {
            // Exit may already have ended the process.
            if (!m_Process.HasExited) m_Process.Kill();
            m_Process.Dispose();
        }

        public static string NewFolder()
        {
            // A folder of its own per call, so recorders of different tests never share files or a
            // database.
            string dir = Path.Combine(Path.GetTempPath(), "QRecordTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
