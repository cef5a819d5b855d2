using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JalbeRen;
using JalbeRen.MKV;
using JalbeRen.Tests;
using QRecord_sd;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using Xunit;

namespace QRecord.Tests
{
    /// <summary>
    /// QRecord_sd.exe (011 hosting 054's CQRecord) recording the camera stand-in.
    /// </summary>
    public class RecorderTests
    {
        /// <summary>
        /// Read after the recorder has ended. Ordering by Begin makes list order time order.
        /// </summary>
        private static List<CQPlayFileMangerData> Files(CQRecordParam param, out List<CQEventManagerData> events)
        {
            List<CQPlayFileMangerData> files;
            using (CQPlayFileManager pm = new CQPlayFileManager())
            {
                pm.Open(param.PlayFileManagerDBName);
                pm.GetAllPlayFile(out files, param.StreamKey);
                pm.GetAllEvents(out events);
            }
            return files.OrderBy(x => x.Begin).ToList();
        }

        [Fact]
        public void RecordsTheCameraIntoMkvFilesListedInThePlayFileDatabaseUntilX()
        {
            string dir = RecorderProcess.NewFolder();
            using (CameraProcess camera = new CameraProcess("User=admin Password=pw"))
            {
                CQRecordParam param = RecorderProcess.Param(camera.Url("/live/ch1"), dir);
                // Two-second files over the seven seconds of recording below give at least two
                // files.
                param.MaxSize_PlayFile = 2;
                param.IsEnablePreviewSnapshot = true;
                List<CQMessgae> messages;
                using (RecorderProcess recorder = new RecorderProcess(param))
                {
                    recorder.WaitFor(RecordStates.Recording);
                    Thread.Sleep(7000);
                    messages = recorder.Exit();
                }
                // The recorder reports Wait before anything else and RecordEnd last, after X.
                Assert.Equal(RecordStates.Wait, messages.First().State);
                Assert.Equal(RecordStates.RecordEnd, messages.Last().State);

                List<CQEventManagerData> events;
                List<CQPlayFileMangerData> files = Files(param, out events);
                Assert.True(files.Count >= 2);
                // Every MKV in the stream folder is listed and nothing more. Sorting by path gives
                // the same order as sorting by Begin.
                Assert.Equal(Directory.GetFiles(param.StreamFolder, "*.mkv").OrderBy(x => x), files.Select(x => x.File));
                // The database keeps milliseconds, hence the 1 ms tolerance.
                Assert.Equal(files[0].Begin, messages.Last().FirstRecordTime, TimeSpan.FromMilliseconds(1));
                for (int i = 0; i < files.Count; i++)
                {
                    CQPlayFileMangerData file = files[i];
                    Assert.False(file.IsRecording);
                    TimeSpan span = file.End - file.Begin;
                    if (i < files.Count - 1)
                    {
                        // Cut at the first key frame at least MaxSize_PlayFile seconds in (one each second).
                        Assert.InRange(span.TotalSeconds, param.MaxSize_PlayFile - 0.5, param.MaxSize_PlayFile + 1.5);
                        // Files follow on with no gap beyond 50 ms.
                        Assert.Equal(file.End, files[i + 1].Begin, TimeSpan.FromMilliseconds(50));
                    }
                    CQMKVReader reader = new CQMKVReader();
                    Assert.True(reader.Open(file.File));
                    Assert.Equal(320u, reader.VideoForamt.biWidth);
                    Assert.Equal(240u, reader.VideoForamt.biHeight);
                    Assert.Equal(8000u, reader.AudioFormat.nSamplesPerSec);
                    // The MKV's own duration agrees with the database span to within 100 ms.
                    Assert.InRange(reader.Duration.TotalMilliseconds - span.TotalMilliseconds, -100, 100);
                    List<CQMediaSampleIndex> video = reader.MediaIndexs.Where(x => x.SampleType == QSampleTypes.Video).ToList();
                    reader.Close();
                    // Each file starts on a key frame, so it decodes on its own. Every video
                    // sample in it must then decode.
                    Assert.True(video[0].IsKeyFrame);
                    Assert.Equal(video.Count, Media.DecodedFrames(file.File));
                    // The preview snapshot: the file's first key frame, raw.
                    Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67 }, File.ReadAllBytes(file.PreviewSnapshotDB).Take(5));
                    // Only the last file of the recording is marked MKVAllInOne.
                    Assert.Equal(i == files.Count - 1 ? CQPlayFileMangerData.MelbetraEdgeTypes.MKVAllInOne : CQPlayFileMangerData.MelbetraEdgeTypes.None, file.MelbetraEdge);
                }
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SeSmAndACommandSwitchEventRecordingAndEventSnapshots()
        {
            string dir = RecorderProcess.NewFolder();
            // The waits below add up to 15 s of recording after Recording, enough for the four or
            // more events asserted later.
            using (CameraProcess camera = new CameraProcess("Trigger=MOTION TriggerEvery=3"))
            {
                CQRecordParam param = RecorderProcess.Param(camera.Url("/live/ch1"), dir);
                List<CQMessgae> messages;
                using (RecorderProcess recorder = new RecorderProcess(param))
                {
                    recorder.WaitFor(RecordStates.Recording);
                    // Continuous files come first.
                    Thread.Sleep(3000);
                    recorder.Send("SE");
                    Thread.Sleep(4000);
                    // The command turns on event snapshots as well. Events stored before it have
                    // no image, as checked below.
                    recorder.Send(new CQRecordCommand() { IsEnableEventRecord = true, IsEnableEventSnapshot = true });
                    Thread.Sleep(5000);
                    // Back to continuous recording, so the files read as C, E, C.
                    recorder.Send("SM");
                    Thread.Sleep(3000);
                    messages = recorder.Exit();
                }
                List<CQEventManagerData> events;
                List<CQPlayFileMangerData> files = Files(param, out events);
                // Continuous, then event recording, then continuous again.
                Assert.Matches("^C+E+C+$", string.Concat(files.Select(x => x.EventRecordState == CQPlayFileMangerData.EventRecordStates.None ? "C" : "E")));
                // An event-recording file is kept when an event falls within it, else it is taken out.
                List<CQPlayFileMangerData> eventfiles = files.Where(x => x.EventRecordState != CQPlayFileMangerData.EventRecordStates.None).ToList();
                foreach (CQPlayFileMangerData file in eventfiles)
                {
                    // Both ends are inclusive: an event exactly at a file's Begin or End counts
                    // for that file.
                    bool hasevent = events.Any(x => x.Time >= file.Begin && x.Time <= file.End);
                    Assert.Equal(hasevent ? CQPlayFileMangerData.EventRecordStates.EventRecord : CQPlayFileMangerData.EventRecordStates.NoEvent, file.EventRecordState);
                    Assert.Equal(hasevent ? CQPlayFileMangerData.CanDeleteStates.No : CQPlayFileMangerData.CanDeleteStates.Yes, file.CanDeleteState);
                }
                // The timing gives both kinds: event files with a trigger in them and event files
                // without one.
                Assert.Contains(eventfiles, x => x.EventRecordState == CQPlayFileMangerData.EventRecordStates.EventRecord);
                Assert.Contains(eventfiles, x => x.EventRecordState == CQPlayFileMangerData.EventRecordStates.NoEvent);

                // Every event stored is told; with snapshots on (the command, not SE/SM) it has its JPEG.
                Assert.True(events.Count >= 4);
                Assert.All(events, x => Assert.Equal("MOTION", x.Name));
                // Both lists are sorted because messages arrive in their own order. Times are
                // compared to within a millisecond.
                Assert.Equal(events.Select(x => x.Time).OrderBy(x => x), messages.SelectMany(x => x.EventDatas).Select(x => x.Time).OrderBy(x => x), new TimeComparer());
                Assert.Contains(events, x => x.ImageL == "");
                List<CQEventManagerData> pictures = events.Where(x => x.ImageL != "").ToList();
                Assert.NotEmpty(pictures);
                Assert.All(pictures, x => Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(x.ImageL).Take(2)));
            }
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Times as the database keeps them (milliseconds).
        /// </summary>
        private sealed class TimeComparer : IEqualityComparer<DateTime>
        {
            /// <summary>
            /// For example, 10:00:00.0004 equals 10:00:00.0000.
            /// </summary>
            public bool Equals(DateTime x, DateTime y) { return Math.Abs((x - y).TotalMilliseconds) < 1; }
            /// <summary>
            /// Constant, so times that are equal within a millisecond but differ in ticks still
            /// hash alike.
            /// </summary>
            public int GetHashCode(DateTime obj) { return 0; }
        }

        [Fact]
        public void ACameraThatRefusesTheLoginOrIsNotThereFailsWithNoFile()
        {
            // A port the system just handed out, then released, so nothing should be listening on
            // it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int closed = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (CameraProcess camera = new CameraProcess("User=admin Password=pw"))
            {
                // A wrong password fails at DESCRIBE. The closed port fails at connect.
                foreach (string url in new[] { camera.Url("/live/ch1", "wrong"), "rtsp://admin:pw@127.0.0.1:" + closed + "/live/ch1" })
                {
                    string dir = RecorderProcess.NewFolder();
                    List<CQMessgae> messages;
                    using (RecorderProcess recorder = new RecorderProcess(RecorderProcess.Param(url, dir)))
                    {
                        recorder.WaitFor(RecordStates.Fail);
                        messages = recorder.Exit();
                    }
                    Assert.Equal(RecordStates.Wait, messages.First().State);
                    // After the leading Wait messages, every message is a Fail.
                    Assert.All(messages.SkipWhile(x => x.State == RecordStates.Wait), x => Assert.Equal(RecordStates.Fail, x.State));
                    Assert.Contains(url.Contains("wrong") ? "DESCRIBE" : "Connect fail", messages.Last().Message);
                    Assert.Empty(Directory.GetFiles(dir, "*.mkv", SearchOption.AllDirectories));
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
