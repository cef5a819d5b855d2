using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IQRecordService;
using JalbeRen;
using JalbeRen.MKV;
using JalbeRen.Tests;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using QRecordComponent.EdgeRecord;
using QRecordUIDB.Define;
using QServer_Interop;
using Xunit;

namespace QRecord.Tests
{
    /// <summary>
    /// 059's QServer supervising QRecord_sd.exe recorders of the camera stand-in, as 040 drives it. One test at a time
    /// (one class): KillAllReocord kills every recorder that this process started through QServer.
    /// </summary>
    public class ServerTests : IQRecordManager_RecordState, IQRecordManager_Overwrite, IQRecordManager_HDD
    {
        /// <summary>
        /// The server pushes and the test reads these lists at overlapping times, so every access
        /// takes the lock.
        /// </summary>
        private readonly List<Tuple<int, RecordStatuss>> m_States = new List<Tuple<int, RecordStatuss>>();
        private readonly List<CQPlayFileMangerData> m_Overwritten = new List<CQPlayFileMangerData>();
        private readonly List<HDDStatus> m_Disks = new List<HDDStatus>();

        public bool Push(CameraStreamData data)
        {
            lock (m_States) m_States.Add(Tuple.Create(data.Key, data.RecordStatus));
            return true;
        }

        public bool Push(CameraStreamData data, CQPlayFileMangerData ow)
        {
            lock (m_Overwritten) m_Overwritten.Add(ow);
            return true;
        }

        public bool Push(List<HDDStatus> data)
        {
            lock (m_Disks) m_Disks.AddRange(data);
            return true;
        }

        private List<RecordStatuss> States(int key)
        {
            // States for one stream key, in the order they were pushed.
            lock (m_States) return m_States.Where(x => x.Item1 == key).Select(x => x.Item2).ToList();
        }

        /// <summary>
        /// Polls every 200 ms. The timeout is checked only after done() returns false, so a late
        /// success still passes.
        /// </summary>
        private static void WaitUntil(Func<bool> done, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// This instance listens for state, overwrite and disk pushes.
        /// </summary>
        private QServer Server()
        {
            QServer server = new QServer();
            server.RecordStateEvents.Add(this);
            server.OverwriteEvents.Add(this);
            server.HDDEvents.Add(this);
            return server;
        }

        private static CameraData Camera(CameraProcess camera, string dir)
        {
            return new CameraData()
            {
                IPData = new IPDevice() { Key = 1, Name = "Door", IP = "127.0.0.1", Port = camera.Port, Account = "admin", Password = "pw" },
                DB_PlayFileManager = Path.Combine(dir, "PlayFileManger.db"),
                RecordFolder = dir + "/",
                SaveDir = dir
            };
        }

        private static CameraStreamData Stream(CameraData parent, CameraProcess camera, int key, int seconds)
        {
            // Channels are numbered from 1 in the order streams are added: 101 becomes channel 1,
            // and 102 becomes channel 2. The URL path and the folder both carry the key.
            CameraStreamData stream = new CameraStreamData() { Key = key, Channel = parent.Streams.Count + 1, Camera_Parent = parent, URL = camera.Url("/live/ch" + key), StreamFolder = Path.Combine(parent.SaveDir, key.ToString()) };
            // File length in seconds.
            stream.RecordRecipe.FileDuration = seconds;
            parent.Streams.Add(stream);
            return stream;
        }

        private static List<CQPlayFileMangerData> Files(CameraData camera, int key)
        {
            List<CQPlayFileMangerData> files;
            using (CQPlayFileManager pm = new CQPlayFileManager())
            {
                pm.Open(camera.DB_PlayFileManager);
                pm.GetAllPlayFile(out files, key);
            }
            return files.OrderBy(x => x.Begin).ToList();
        }

        [Fact]
        public void AddRecordOfTwoStreamsRecordsBothAndRemoveRecordStopsOne()
        {
            // A fresh instance, so its lists hold only this test's pushes.
            TestSupport.ProgramFolder.Run(() => new ServerTests().AddRecordOfTwoStreamsRecordsBothAndRemoveRecordStopsOneIn());
        }

        private void AddRecordOfTwoStreamsRecordsBothAndRemoveRecordStopsOneIn()
        {
            string dir = RecorderProcess.NewFolder();
            using (CameraProcess process = new CameraProcess("User=admin Password=pw"))
            {
                QServer server = Server();
                CameraData camera = Camera(process, dir);
                CameraStreamData one = Stream(camera, process, 101, 2), two = Stream(camera, process, 102, 2);
                Assert.True(server.AddRecord(one, false, false, false));
                Assert.True(server.AddRecord(two, false, false, false));
                WaitUntil(() => States(101).Contains(RecordStatuss.Recording) && States(102).Contains(RecordStatuss.Recording), 60);
                WaitUntil(() => Files(camera, 101).Count >= 2 && Files(camera, 102).Count >= 2, 60);
                // Pause is the first state the server reports for a stream.
                Assert.Equal(RecordStatuss.Pause, States(101).First());

                server.RemoveRecord(one.URL);
                WaitUntil(() => States(101).Contains(RecordStatuss.RecordEnd), 60);
                List<CQPlayFileMangerData> stopped = Files(camera, 101), going = Files(camera, 102);
                Assert.All(stopped, x => Assert.False(x.IsRecording));
                // Three seconds longer: the removed stream's last End must stay put while the
                // other stream's keeps moving.
                Thread.Sleep(3000);
                Assert.Equal(stopped.Last().End, Files(camera, 101).Last().End);
                Assert.True(Files(camera, 102).Last().End > going.Last().End);
                // The stopped stream's folder holds exactly its listed files.
                Assert.Equal(Directory.GetFiles(one.StreamFolder).OrderBy(x => x), stopped.Select(x => x.File));
                // Removing one stream does not end the other.
                Assert.DoesNotContain(RecordStatuss.RecordEnd, States(102));

                server.RemoveRecord(two.URL);
                WaitUntil(() => States(102).Contains(RecordStatuss.RecordEnd), 60);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ARecorderThatDiesIsRestarted()
        {
            TestSupport.ProgramFolder.Run(() => new ServerTests().ARecorderThatDiesIsRestartedIn());
        }

        private void ARecorderThatDiesIsRestartedIn()
        {
            string dir = RecorderProcess.NewFolder();
            using (CameraProcess process = new CameraProcess("User=admin Password=pw"))
            {
                QServer server = Server();
                CameraData camera = Camera(process, dir);
                CameraStreamData stream = Stream(camera, process, 101, 2);
                server.AddRecord(stream, false, false, false);
                WaitUntil(() => States(101).Contains(RecordStatuss.Recording), 60);
                int before = States(101).Count;
                QServer.KillAllReocord();
                // Recorded after the kill, so the file check below can only be met by files from
                // the restarted recorder.
                DateTime killed = DateTime.Now;
                // No message for a minute: stopped, then started again 30 s later.
                WaitUntil(() => States(101).Skip(before).SkipWhile(x => x != RecordStatuss.Wait).Contains(RecordStatuss.Recording), 150);
                // A file that begins more than 60 s after the kill shows the new recorder is
                // writing.
                WaitUntil(() => Files(camera, 101).Any(x => x.Begin > killed.AddSeconds(60)), 30);
                server.RemoveRecord(stream.URL);
                WaitUntil(() => States(101).Contains(RecordStatuss.RecordEnd), 60);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AFullOverwritePartitionLosesTheOldestFilesOfA30MinuteBatch()
        {
            TestSupport.ProgramFolder.Run(() => new ServerTests().AFullOverwritePartitionLosesTheOldestFilesOfA30MinuteBatchIn());
        }

        private void AFullOverwritePartitionLosesTheOldestFilesOfA30MinuteBatchIn()
        {
            string dir = RecorderProcess.NewFolder();
            using (CameraProcess process = new CameraProcess("User=admin Password=pw"))
            {
                QServer server = Server();
                CameraData camera = Camera(process, dir);
                CameraStreamData stream = Stream(camera, process, 101, 2);
                // Four old files of 10 minutes: three within 40 minutes of the oldest, one two hours later.
                DateTime old = DateTime.Now.AddHours(-3);
                List<string> files = new List<string>();
                Directory.CreateDirectory(stream.StreamFolder);
                using (CQPlayFileManager pm = new CQPlayFileManager())
                {
                    pm.Open(camera.DB_PlayFileManager);
                    foreach (int minutes in new[] { 0, 10, 20, 140 })
                    {
                        string file = Path.Combine(stream.StreamFolder, minutes + ".mkv");
                        File.WriteAllBytes(file, new byte[10]);
                        // Ten-byte files are enough: only their database entries and their
                        // existence are checked.
                        pm.AddNewPlayFile(101, old.AddMinutes(minutes), old.AddMinutes(minutes + 10), file, CQPlayFileMangerData.EventRecordStates.None, 0, 0, "", CQPlayFileMangerData.MelbetraEdgeTypes.None);
                        files.Add(file);
                    }
                    // The seeded entries now count as finished files, open to overwrite.
                    pm.ClearIsRecording();
                }
                server.AddRecord(stream, false, false, false);
                WaitUntil(() => States(101).Contains(RecordStatuss.Recording), 60);
                // Upper case, as the server reports HDDName.
                string root = Directory.GetDirectoryRoot(dir).ToUpperInvariant();
                server.UpdateOverWritePartition(new List<string>() { root });
                long space = server.ChannelMinSpace;
                // The required space is raised so the partition counts as full. It is restored
                // once three files are gone, so no more are taken.
                server.ChannelMinSpace = long.MaxValue / 4;
                WaitUntil(() => { lock (m_Overwritten) return m_Overwritten.Count >= 3; }, 30);
                server.ChannelMinSpace = space;

                // The files at 0, 10 and 20 minutes go, oldest first. The file at 140 minutes is
                // not in that batch.
                lock (m_Overwritten) Assert.Equal(files.Take(3), m_Overwritten.Select(x => x.File).OrderBy(x => x));
                lock (m_Disks) Assert.Contains(m_Disks, x => x.HDDName == root && x.HDDState == HDDStatus.HDDStates.Overwrite);
                Assert.All(files.Take(3), x => Assert.False(File.Exists(x)));
                Assert.True(File.Exists(files[3]));
                List<string> listed = Files(camera, 101).Select(x => x.File).ToList();
                // Of the seeded files, only the one at 140 minutes is still listed. The new
                // recording is listed as well.
                Assert.Equal(files.Skip(3), listed.Intersect(files));
                Assert.True(listed.Count > 1);

                server.RemoveRecord(stream.URL);
                WaitUntil(() => States(101).Contains(RecordStatuss.RecordEnd), 60);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ARecoveryWritesTheFramesAfterItsLastKeyFrame()
        {
            string dir = RecorderProcess.NewFolder();
            using (CameraProcess process = new CameraProcess(""))
            {
                // From a whole minute the camera's recording has a key frame each second, 25 frames a second: the range
                // ends 12 frames after the key frame at 2 s.
                DateTime begin = DateTime.Now.AddMinutes(-2);
                // Truncated to a whole minute. For example, 10:31:47.3 becomes 10:31:00.
                begin = begin.AddTicks(-(begin.Ticks % TimeSpan.TicksPerMinute));
                CQEdgeParam param = new CQEdgeParam() { IP = "127.0.0.1", Port = process.Port, Begin = begin, End = begin.AddSeconds(2.5), SQLiteDB = Path.Combine(dir, "PlayFileManger.db"), StreamFolder = Path.Combine(dir, "101"), StreamKey = 101, MaxSize_PlayFile = 30, Width = 320, Height = 240 };
                CQToMKV mkv = new CQToMKV();
                Assert.True(mkv.Start(param, null));
                mkv.Stop();

                List<CQPlayFileMangerData> files;
                using (CQPlayFileManager pm = new CQPlayFileManager())
                {
                    pm.Open(param.SQLiteDB);
                    pm.GetAllPlayFile(out files, 101);
                }
                CQPlayFileMangerData file = Assert.Single(files);
                // The key frame at 2 s plus 12 frames of 40 ms gives 2.48 s.
                Assert.Equal(begin.AddSeconds(2.48), file.End);
                CQMKVReader reader = new CQMKVReader();
                Assert.True(reader.Open(file.File));
                // Frames at 0, 40, … 2480 ms: 62 intervals plus one gives 63 frames.
                Assert.Equal(63, reader.MediaIndexs.Count(x => x.SampleType == QSampleTypes.Video));
                reader.Close();
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AfterARestartTheGapIsRecoveredFromTheCamerasOwnRecording()
        {
            TestSupport.ProgramFolder.Run(() => new ServerTests().AfterARestartTheGapIsRecoveredFromTheCamerasOwnRecordingIn());
        }

        private void AfterARestartTheGapIsRecoveredFromTheCamerasOwnRecordingIn()
        {
            string dir = RecorderProcess.NewFolder();
            using (CameraProcess process = new CameraProcess("User=admin Password=pw"))
            {
                QServer server = Server();
                CameraData camera = Camera(process, dir);
                CameraStreamData stream = Stream(camera, process, 101, 30);
                // The last file recorded before the gap: the recorder's own MKV (320x240), up to a minute ago.
                DateTime gap = DateTime.Now.AddSeconds(-60);
                Directory.CreateDirectory(stream.StreamFolder);
                string last = Path.Combine(stream.StreamFolder, "last.mkv");
                CQMKVWriter writer = new CQMKVWriter();
                // NAL types 7 and 8 are the H.264 sequence and picture parameter sets.
                writer.AddVideo_H264(320, 240, new TimeSpan(), CQMKVWriter.BuildH264Codecdata(Media.Nal(7), Media.Nal(8)));
                using (FileStream file = new FileStream(last, FileMode.Create))
                {
                    writer.Open(file);
                    writer.WriteNextSample(Media.Sample(Media.H264Frames()[0].Avcc(), QSampleTypes.Video, 1, true, new TimeSpan(), Media.FrameDuration));
                    writer.Close();
                }
                using (CQPlayFileManager pm = new CQPlayFileManager())
                {
                    pm.Open(camera.DB_PlayFileManager);
                    // Entered as MKVAllInOne and ending at the gap. After recovery it must read
                    // None.
                    pm.AddNewPlayFile(101, gap.AddSeconds(-10), gap, last, CQPlayFileMangerData.EventRecordStates.None, 0, 0, "", CQPlayFileMangerData.MelbetraEdgeTypes.MKVAllInOne);
                    pm.ClearIsRecording();
                }

                // Unlike the other tests, the last flag is set here.
                server.AddRecord(stream, false, false, true);
                WaitUntil(() => Files(camera, 101).Count >= 2, 60);
                server.RemoveRecord(stream.URL);
                WaitUntil(() => stream.EdgeStatus == EdgeStatuss.Success || stream.EdgeStatus == EdgeStatuss.Fail, 120);
                Assert.Equal(EdgeStatuss.Success, stream.EdgeStatus);
                Assert.Equal(100, stream.EdgePrecent);

                List<CQPlayFileMangerData> files = Files(camera, 101);
                // The first file of the new recording: not recovered, and not the seeded file.
                DateTime first = files.First(x => x.MelbetraEdge != CQPlayFileMangerData.MelbetraEdgeTypes.Origin && x.File != last).Begin;
                List<CQPlayFileMangerData> recovered = files.Where(x => x.MelbetraEdge == CQPlayFileMangerData.MelbetraEdgeTypes.Origin).ToList();
                // Files of up to 30 s from the first key frame after the gap's start to the new recording's first.
                Assert.True(recovered.Count >= 2);
                // Recovery starts at the first key frame at or after the gap's start. With one key
                // frame each second, that is within 1.5 s of it.
                Assert.InRange(recovered.First().Begin, gap.AddMilliseconds(-1), gap.AddSeconds(1.5));
                Assert.InRange(recovered.Last().End, first.AddSeconds(-1.5), first);
                Assert.Equal(CQPlayFileMangerData.MelbetraEdgeTypes.None, files.First(x => x.File == last).MelbetraEdge);
                foreach (CQPlayFileMangerData file in recovered)
                {
                    Assert.EndsWith("_edge_record.mkv", file.File);
                    // FileDuration 30, plus a second of slack.
                    Assert.InRange((file.End - file.Begin).TotalSeconds, 0.1, 31);
                    CQMKVReader reader = new CQMKVReader();
                    Assert.True(reader.Open(file.File));
                    Assert.Equal(320u, reader.VideoForamt.biWidth);
                    int frames = reader.MediaIndexs.Count(x => x.SampleType == QSampleTypes.Video);
                    reader.Close();
                    Assert.Equal(frames, Media.DecodedFrames(file.File));
                }
            }
            Directory.Delete(dir, true);
        }
    }
}
