extern alias Record;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using AVC2AVI_Interop;
using JalbeRen.Tests;
using MELBETRA.CGI;
using PlaybackSkin.UI;
using QRecordService.Define;
using QRecordService.Tests;
using Xunit;
using QuickPlayContent = QuickPlay.Define.QuickPlayContent;
using RecordCGI = Record::PlayBack.QRecordCGI;

namespace Playback.Tests
{
    /// <summary>
    /// The recorder clients of 047 (the storage CGI of its calendar) and of 060 (the quick play's download) against
    /// the recording server on 127.0.0.1, whose channel 1 recorded from T0 for a minute; channel 2 recorded nothing.
    /// </summary>
    [Collection("Recorder")]
    public class EagleEyesTests
    {
        private readonly Recorder r;
        private static readonly DateTime T0 = Recorder.T0;

        public EagleEyesTests(Recorder recorder)
        {
            r = recorder;
        }

        [Fact]
        public void CalendarListsTheDaysAndMinutesRecordedOnTheChosenChannels()
        {
            CGI cgi = new CGI() { IP = "127.0.0.1", Port = r.Port, Account = "admin", Password = "pw" };
            // Channel 2 answers "day=-1" (none).
            cgi.Channels.AddRange(new[] { 1, 2 });
            List<DateTime> days;
            Assert.Equal(CGI.Enum_QueryResult.QUERY_SUCCESS, cgi.IsDataForDay(T0, out days));
            Assert.Equal(T0.Date, Assert.Single(days));
            List<CGI.CQRecordRange> ranges;
            Assert.Equal(CGI.Enum_QueryResult.QUERY_SUCCESS, cgi.IsDataForMin(T0, out ranges));
            CGI.CQRecordRange range = Assert.Single(ranges);
            Assert.Equal(new[] { T0, T0.AddMinutes(1) }, new[] { range.Begin, range.End });
        }

        [Fact]
        public void QuickPlayDownloadsTheWindowAroundThePlayTime()
        {
            // The change dialog's window: 30 s either side of the play time (10 s into the recording).
            ChangePrePostAlramUI window = new ChangePrePostAlramUI(T0.AddSeconds(10));
            RecordCGI cgi = new RecordCGI() { IP = "127.0.0.1", Port = r.Port, Account = "admin", Password = "pw", Key = 11 };
            string url = cgi.Download(new List<RecordData>() { new RecordData(window.PreTime, window.PostTime, "") });
            byte[] clip = new WebClient().DownloadData(url);
            // The AVI holds the recorded part of the window, 40 s at 25 frames a second (avih dwTotalFrames).
            Assert.Equal(1000, BitConverter.ToInt32(clip, 48));
        }

        [Fact]
        public void QuickPlayBacksUpItsClipAsAnAviOfAllItsFrames()
        {
            // The downloaded clip (an MP4) is made raw H.264 for the AVI conversion of 004 (the converter beside the
            // program), as the quick play's backup does.
            TestSupport.ProgramFolder.Use();
            RecordCGI cgi = new RecordCGI() { IP = "127.0.0.1", Port = r.Port, Account = "admin", Password = "pw", Key = 11 };
            QuickPlayContent content = new QuickPlayContent() { FileName = Path.Combine(r.Dir, "QQRRR.mp4") };
            Assert.True(cgi.DownloadDelegate(new List<RecordData>() { new RecordData(T0.AddSeconds(2), T0.AddSeconds(6), "") }, content.FileName));
            content.SaveAVC();
            CQAVITestODS job = new CQAVITestODS() { OutputAVI = Path.Combine(r.Dir, "clip.avi") };
            job.AVCs.Add(content.FileName1);
            Assert.True(new AVC2AVI().TransfomeAVI_NoOSD(job, Path.Combine(r.Dir, "Play30Tr.txt"), TimeSpan.FromMinutes(5)));
            Assert.Equal(Media.DecodedFrames(content.FileName), Media.DecodedFrames(job.OutputAVI));
        }
    }
}
