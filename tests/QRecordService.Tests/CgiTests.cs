using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using JalbeRen;
using JalbeRen.AVI;
using JalbeRen.MKV;
using JalbeRen.MP4;
using JalbeRen.Tests;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using Newtonsoft.Json.Linq;
using QRecordService.Define;
using Xunit;

namespace QRecordService.Tests
{
    /// <summary>
    /// The recorder's CGI API through the listener and CQRecordService.
    /// </summary>
    [Collection("Recorder")]
    public class CgiTests
    {
        private readonly Recorder r;
        private static readonly DateTime T0 = Recorder.T0;

        public CgiTests(Recorder recorder)
        {
            r = recorder;
        }

        private T Xml<T>(XmlSerializer xml, string url)
        {
            Answer answer = r.Request(url);
            Assert.Equal(200, answer.Code);
            Assert.StartsWith("text/xml", answer.Headers["Content-Type"]);
            return (T)xml.Deserialize(new MemoryStream(answer.Body));
        }

        [Fact]
        public void DeviceListIsXmlOrJsonByAcceptWithIdsByKeyOrChannel()
        {
            CQRecordDevices devices = Xml<CQRecordDevices>(new CQRecordDevicesSerializer(), "/GetDeviceList.cgi?IDTypes=Key");
            CQRecordDevice device = Assert.Single(devices.Devices);
            Assert.Equal(new object[] { 11, "Door", "127.0.0.1", "admin" }, new object[] { device.ID, device.Name, device.IP, device.Account });
            Assert.Equal(new[] { 101, 102 }, device.Streams.Select(x => x.ID));
            Assert.Equal(7, device.Streams[0].RecordRecipeID);

            Answer answer = r.Request("/GetDeviceList.cgi", "Accept: application/json\r\n");
            Assert.StartsWith("application/json", answer.Headers["Content-Type"]);
            JToken json = JObject.Parse(answer.Text)["Devices"][0];
            Assert.Equal(1, (int)json["ID"]);
            Assert.Equal(2, (int)json["Streams"][1]["ID"]);
        }

        [Fact]
        public void RecordsAreSearchedByDayAsFilesOrOneRangeAndTheirDaysListed()
        {
            CQSearchRecordResult files = Xml<CQSearchRecordResult>(new CQSearchRecordResultSerializer(), "/SearchRecordByDay.cgi?Key=11,Date=2017/04/19");
            CQSearchRecordGroup group = Assert.Single(files.Datas);
            Assert.Equal(11, group.ID);
            Assert.Equal(Enumerable.Range(0, Recorder.FileCount).Select(f => Path.Combine(r.Dir, f + ".mkv")), group.Records.Select(x => x.File));
            Assert.Equal(T0.AddSeconds(50), group.Records.Last().Begin);
            // A group without a date, such as the empty one before a leading ampersand, is skipped.
            CQSearchRecordResult skipped = Xml<CQSearchRecordResult>(new CQSearchRecordResultSerializer(), "/SearchRecordByDay.cgi?&Key=11,Date=2017/04/19");
            Assert.Equal(group.Records.Select(x => x.File), Assert.Single(skipped.Datas).Records.Select(x => x.File));

            CQSearchRecordResult range = Xml<CQSearchRecordResult>(new CQSearchRecordResultSerializer(), "/SearchRecordByDay.cgi?CH=1,Date=2017/04/19,IsOnlyDateTimeRange=True");
            RecordData all = Assert.Single(range.Datas[0].Records);
            Assert.Equal(new[] { T0, T0.AddMinutes(1) }, new[] { all.Begin, all.End });

            CQSearchOldDateResult dates = Xml<CQSearchOldDateResult>(new CQSearchOldDateResultSerializer(), "/SearchOldDate.cgi?Key=11");
            Assert.Equal(T0.Date, Assert.Single(dates.Datas[0].RecordDates));
        }

        [Fact]
        public void EventsAreSearchedByDayAndBackFromATimeAndTheirImageSent()
        {
            CQSearchEventResult day = Xml<CQSearchEventResult>(new CQSearchEventResultSerializer(), "/SearchEventByDay.cgi?Key=11,Date=2017/04/19");
            Assert.Equal(new[] { "Motion", "PIR" }, day.Datas[0].Events.Select(x => x.Name));
            Assert.Equal(r.Events.Select(x => x.Time), day.Datas[0].Events.Select(x => x.Time));
            CQSearchEventResult skipped = Xml<CQSearchEventResult>(new CQSearchEventResultSerializer(), "/SearchEventByDay.cgi?&Key=11,Date=2017/04/19");
            Assert.Equal(r.Events.Select(x => x.Time), Assert.Single(skipped.Datas).Events.Select(x => x.Time));

            CQSearchEventResult back = Xml<CQSearchEventResult>(new CQSearchEventResultSerializer(), "/SearchEvent.cgi?Key=11,Time=2017/04/19 10:00:30,Count=1");
            EventData last = Assert.Single(back.Datas[0].Events);
            Assert.Equal("PIR", last.Name);

            Answer image = r.Request("/GetEventImage.cgi?Key=11,EventKey=" + last.SnapshotID);
            Assert.Equal("image/jpeg", image.Headers["Content-Type"]);
            Assert.Equal(r.EventImage, image.Body);
        }

        [Fact]
        public void RecordStatusAndDiskStatusAreListed()
        {
            CameraRecordStatuss status = Xml<CameraRecordStatuss>(new CameraRecordStatussSerializer(), "/GetAllRecordStatus.cgi");
            Assert.Equal(11, status.RecordStatus[0].ID);
            Assert.Equal(new[] { QRecordUIDB.Define.RecordStatuss.Record, QRecordUIDB.Define.RecordStatuss.Stop }, status.RecordStatus[0].StreamStatus.Select(x => x.Status).ToArray());

            CQHDDStatusChange_Push hdd = Xml<CQHDDStatusChange_Push>(new CQHDDStatusChange_PushSerializer(), "/GetHDDStatus.cgi");
            CQHDDStatusChange_PushData disk = Assert.Single(hdd.HDDs);
            Assert.Equal(Directory.GetDirectoryRoot(r.Dir), disk.Name);
            Assert.True(disk.Total > 0 && disk.Free > 0);
        }

        [Fact]
        public void SnapshotOfATimeIsAJpegMadeByFFmpeg()
        {
            // Without SUBKEY or STREAM the stream of the lowest key is taken.
            Answer answer = r.Request("/GetSnapshot.cgi?Key=11,Time=2017/04/19 10:00:12");
            Assert.Equal("image/jpeg", answer.Headers["Content-Type"]);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, answer.Body.Take(2));
        }

        [Fact]
        public void PlaybackDataIsAnMkvOfTheGopsFromTheTime()
        {
            Answer answer = r.Request("/GetPlaybackData.cgi?Key=11,Time=2017/04/19 10:00:01,GOPCOUNT=2");
            Assert.Equal("video/x-matroska", answer.Headers["Content-Type"]);
            // The recording that the answer was read from is closed again.
            new FileStream(Path.Combine(r.Dir, "0.mkv"), FileMode.Open, FileAccess.Read, FileShare.None).Close();
            string file = Path.Combine(r.Dir, "data.mkv");
            File.WriteAllBytes(file, answer.Body);
            CQMKVReader reader = new CQMKVReader();
            reader.Open(file);
            CQMediaSample sample = new CQMediaSample();
            var video = new System.Collections.Generic.List<byte[]>();
            while (!reader.IsEnd())
            {
                reader.GetNextSample(sample);
                if (sample.Index.SampleType == QSampleTypes.Video)
                {
                    video.Add(sample.Frame.ToArray());
                }
            }
            reader.Close();
            // From the key frame before 1 s (frame 20, at 0.84 s), two GOPs of 10 frames.
            Assert.Equal(Enumerable.Range(20, 20).Select(i => Recorder.Frame(i).Avcc()), video);
        }

        [Fact]
        public void BackupOfARangeIsAnAviOrAnMp4WithTheFramesOfTheRange()
        {
            // From the key frame at 8.04 s to the one at 12.04 s (the recordings stamp each frame with its end): the last
            // 50 frames of the first file and the first 50 of the second.
            string url = "/Backup.cgi?Key=11,Begin=2017/04/19 10:00:08.04,End=2017/04/19 10:00:12.04";
            var frames = Enumerable.Range(200, 100).Select(Recorder.Frame).ToList();

            Answer avi = r.Request(url);
            Assert.Equal(200, avi.Code);
            Assert.Equal("attachment;filename=2017-04-19 10_00_08-2017-04-19 10_00_12.avi", avi.Headers["Content-Disposition"]);
            string file = Path.Combine(r.Dir, "backup.avi");
            File.WriteAllBytes(file, avi.Body);
            CQAVIReader aviReader = new CQAVIReader();
            Assert.True(aviReader.Open(file));
            var video = new System.Collections.Generic.List<byte[]>();
            int audio = 0;
            while (!aviReader.IsEnd())
            {
                CQMediaSample sample = new CQMediaSample();
                aviReader.GetNextSample(sample);
                if (sample.Index.SampleType == QSampleTypes.Video)
                {
                    video.Add(sample.Frame.ToArray());
                }
                else
                {
                    audio++;
                }
            }
            aviReader.Close();
            // The AVI index counts the pad byte of an odd-sized chunk.
            Assert.Equal(frames.Select(x => x.AnnexB().Concat(new byte[x.AnnexB().Length & 1]).ToArray()), video);
            Assert.Equal(100, audio);

            Answer mp4 = r.Request(url, "Content-Type: video/mp4\r\n");
            Assert.EndsWith(".mp4", mp4.Headers["Content-Disposition"]);
            file = Path.Combine(r.Dir, "backup.mp4");
            File.WriteAllBytes(file, mp4.Body);
            CQMP4Reader mp4Reader = new CQMP4Reader();
            mp4Reader.Open(file);
            var samples = mp4Reader.MediaIndexs.Select(x => { var m = new MemoryStream(); bool key; mp4Reader.GetNextVideo(m, out key); return m.ToArray(); }).ToList();
            mp4Reader.Close();
            Assert.Equal(frames.Select(x => x.Avcc()), samples);
            Assert.Equal(100, Media.DecodedFrames(file));
        }

        [Fact]
        public void EmulatedRecorderAnswersLoginAndListsRecordedDaysAndMinutesOncePerChannel()
        {
            Assert.StartsWith("0\nOK\n", r.Request("/Login.cgi").Text);

            Answer day = r.Request("/cgi-bin/supervisor/NetworkBk.cgi?action=query&type=record_day&channel=1 2&start_time=2017 4 1");
            Assert.Equal("0\nOK\nday=19;&channel=1\nday=-1;&channel=2\n", day.Text);

            // One minute recorded from 10:00: the first 4-minute digit of hour 10 is 1.
            Answer min = r.Request("/cgi-bin/supervisor/NetworkBk.cgi?action=query&type=record_min&channel=1&start_time=2017 4 19");
            string hours = string.Concat(Enumerable.Range(0, 24).Select(h => (h == 10 ? "1" + new string('0', 14) : new string('0', 15)) + "0;"));
            Assert.Equal("0\nOK\nmin=" + hours + "&channel=1\n", min.Text);
        }

        [Fact]
        public void UnknownCgiBadArgumentsAndMissingRecordsGetTheirAnswers()
        {
            Answer unknown = r.Request("/Nothing.cgi?Key=11");
            Assert.Equal(200, unknown.Code);
            Assert.Empty(unknown.Body);
            Assert.Equal(400, r.Request("/Backup.cgi?Key=11").Code);
            Assert.Equal(404, r.Request("/Backup.cgi?Key=11,Begin=2017/04/20 10:00:00,End=2017/04/20 10:01:00").Code);
            Assert.Equal(501, r.Request("/GetDeviceList.cgi", "", "PUT", "").Code);
        }
    }
}
