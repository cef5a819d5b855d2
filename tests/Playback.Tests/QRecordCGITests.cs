extern alias Record;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PlayBack;
using QRecordService.Define;
using QRecordService.Tests;
using Xunit;
using RecordCGI = Record::PlayBack.QRecordCGI;

namespace Playback.Tests
{
    /// <summary>
    /// The recorder clients PlayBack.QRecordCGI of 037 and of 044 (PlaybackSkin_Record) against the recording server
    /// on 127.0.0.1, whose camera (key 11, streams 101 and 102) recorded from T0 for a minute with a Motion event at
    /// 5 s and a PIR event at 25 s.
    /// </summary>
    [Collection("Recorder")]
    public class QRecordCGITests
    {
        private readonly Recorder r;
        private static readonly DateTime T0 = Recorder.T0;

        public QRecordCGITests(Recorder recorder)
        {
            r = recorder;
        }

        private QRecordCGI Client()
        {
            return new QRecordCGI() { IP = "127.0.0.1", Port = r.Port, Account = "admin", Password = "pw", Key = 11 };
        }

        private static string Head(string file, int offset, int count)
        {
            return Encoding.ASCII.GetString(File.ReadAllBytes(file), offset, count);
        }

        [Fact]
        public void SearchesListTheDeviceItsRecordedDayAndRangeAndItsEventsByType()
        {
            QRecordCGI cgi = Client();
            List<CQRecordDevice> devices;
            Assert.True(cgi.GetDeviceList(out devices));
            Assert.Equal(11, Assert.Single(devices).ID);

            CQSearchOldDateResult dates;
            Assert.True(cgi.SearchOldDate(out dates));
            Assert.Equal(T0.Date, Assert.Single(dates.Datas[0].RecordDates));

            CQSearchRecordResult records;
            Assert.True(cgi.SearchRecordByDay(T0, out records));
            RecordData range = Assert.Single(records.Datas[0].Records);
            Assert.Equal(new[] { T0, T0.AddMinutes(1) }, new[] { range.Begin, range.End });

            CQSearchEventResult events;
            Assert.True(cgi.SearchEventByDay(T0, out events));
            Assert.Equal(new[] { "Motion", "PIR" }, events.Datas[0].Events.Select(x => x.Name));

            // Back from a time: Motion only by default; each type asked once.
            Assert.True(cgi.SearchEvent(T0.AddSeconds(30), 10, out events));
            Assert.Equal(new[] { "Motion" }, events.Datas[0].Events.Select(x => x.Name));
            cgi.SearchEventType.AddRange(new[] { QRecordCGI.SearchEventTypes.PIR, QRecordCGI.SearchEventTypes.Motion });
            Assert.True(cgi.SearchEvent(T0.AddSeconds(30), T0.AddSeconds(60), 10, out events));
            Assert.Equal(new[] { "PIR", "Motion" }, events.Datas[0].Events.Select(x => x.Name));
        }

        [Fact]
        public void DownloadSavesTheRangesAsAviOrAsMp4ByTheNameAndReportsProgress()
        {
            QRecordCGI cgi = Client();
            var progress = new List<long[]>();
            object pp = new object();
            cgi.OnDownloadProcess += (value, size, param) => { Assert.Same(pp, param); progress.Add(new[] { value, size }); return true; };
            var ranges = new List<RecordData>() { new RecordData(T0.AddSeconds(2), T0.AddSeconds(6), ""), new RecordData(T0.AddSeconds(30), T0.AddSeconds(34), "") };

            // A name without an extension gets ".avi".
            string avi = Path.Combine(r.Dir, "clip");
            Assert.True(cgi.DownloadDelegate(ranges, avi, pp));
            Assert.Equal("RIFF", Head(avi + ".avi", 0, 4));
            Assert.Equal("AVI ", Head(avi + ".avi", 8, 4));
            long[] last = progress.Last();
            Assert.Equal(new FileInfo(avi + ".avi").Length, last[0]);
            Assert.Equal(last[0], last[1]);

            string mp4 = Path.Combine(r.Dir, "clip.mp4");
            Assert.True(cgi.DownloadDelegate(ranges, mp4, pp));
            Assert.Equal("ftyp", Head(mp4, 4, 4));
        }

        [Fact]
        public void UnreachableRecorderGivesFalseAndEmptyResults()
        {
            QRecordCGI cgi = Client();
            cgi.Port = Recorder.FreePort();
            List<CQRecordDevice> devices;
            CQSearchRecordResult records;
            Assert.False(cgi.GetDeviceList(out devices));
            Assert.Empty(devices);
            Assert.False(cgi.SearchRecordByDay(T0, out records));
            Assert.Empty(records.Datas);
            Assert.False(cgi.DownloadDelegate(new List<RecordData>() { new RecordData(T0, T0.AddSeconds(5), "") }, Path.Combine(r.Dir, "none"), null));
        }

        [Fact]
        public void RecordClientSearchesAndDownloadsTheMp4ItsNameAsks()
        {
            RecordCGI cgi = new RecordCGI() { IP = "127.0.0.1", Port = r.Port, Account = "admin", Password = "pw", Key = 11 };
            CQSearchRecordResult records;
            Assert.True(cgi.SearchRecordByDay(T0, out records));
            Assert.Equal(T0.AddMinutes(1), Assert.Single(records.Datas[0].Records).End);
            CQSearchEventResult events;
            Assert.True(cgi.SearchEventByDay(T0, out events));
            Assert.Equal(2, events.Datas[0].Events.Count);

            var ranges = new List<RecordData>() { new RecordData(T0.AddSeconds(2), T0.AddSeconds(6), "") };
            // The playback URL gives the AVI of the ranges.
            byte[] played = new WebClient().DownloadData(cgi.Download(ranges));
            Assert.Equal("AVI ", Encoding.ASCII.GetString(played, 8, 4));

            long done = 0, total = -1;
            cgi.OnDownloadProcess += (value, size) => { done = value; total = size; return true; };
            string mp4 = Path.Combine(r.Dir, "record.mp4");
            Assert.True(cgi.DownloadDelegate(ranges, mp4));
            Assert.Equal("ftyp", Head(mp4, 4, 4));
            Assert.Equal(new FileInfo(mp4).Length, done);
            Assert.Equal(done, total);
        }

        [Fact]
        public void RecordClientDownloadOntoAFullDiskGivesFalseAndLetsTheConnectionGo()
        {
            TcpListener recorder = new TcpListener(IPAddress.Loopback, 0);
            recorder.Start();
            Task served = Task.Run(() =>
            {
                using (TcpClient client = recorder.AcceptTcpClient())
                {
                    NetworkStream ns = client.GetStream();
                    byte[] buf = new byte[4096];
                    ns.Read(buf, 0, buf.Length);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000000\r\n\r\n" + new string('x', 65536));
                    ns.Write(head, 0, head.Length);
                    // Ends when the client closes the connection.
                    try { ns.Read(buf, 0, buf.Length); } catch (IOException) { }
                }
            });
            RecordCGI cgi = new RecordCGI() { IP = "127.0.0.1", Port = ((IPEndPoint)recorder.LocalEndpoint).Port, Account = "admin", Password = "pw", Key = 11 };

            // /dev/full takes the file and fails every write with a full disk.
            Assert.False(cgi.DownloadDelegate(new List<RecordData>() { new RecordData(T0, T0.AddSeconds(5), "") }, "/dev/full"));
            Assert.True(served.Wait(5000));
            recorder.Stop();
        }
    }
}
