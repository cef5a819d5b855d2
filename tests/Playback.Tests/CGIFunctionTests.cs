using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using PlayBack.CGI;
using PlayBack.Define;
using QRecordService.Tests;
using Xunit;

namespace Playback.Tests
{
    /// <summary>
    /// The playback timeline's recorder client (043's CGIFunction) against the recording server on 127.0.0.1 as an
    /// NVR: its camera (channel 1) recorded from T0 for a minute, with a Motion event at 5 s and a PIR event at 25 s.
    /// </summary>
    [Collection("Recorder")]
    public class CGIFunctionTests
    {
        private readonly Recorder r;
        private static readonly DateTime T0 = Recorder.T0;

        public CGIFunctionTests(Recorder recorder)
        {
            r = recorder;
        }

        [Fact]
        public void SearchesFindTheRecordedMonthDayMinutesAndEventsAndTheDownloadAnswers()
        {
            CGIFunction cgi = new CGIFunction() { IP = "127.0.0.1", Port = r.Port, Username = "admin", Password = "pw", Channel = 1 };
            // The download answers with the recording. The recorder routes a connection by its first request and the
            // clients keep theirs open, so it is asked on a new one.
            ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:" + r.Port)).CloseConnectionGroup("");
            bool hasdata;
            Assert.True(cgi.Test(T0, 0, out hasdata));
            Assert.True(hasdata);

            List<DateTime> months, days;
            Assert.Equal(CGIFunction.Enum_QueryResult.OK, cgi.IsDataForMonth(new DateTime(2017, 1, 1), "1", out months));
            Assert.Equal(new[] { new DateTime(2017, 4, 1) }, months);
            Assert.Equal(CGIFunction.Enum_QueryResult.OK, cgi.IsDataForDay(months[0], "1", out days));
            Assert.Equal(new[] { T0.Date }, days);

            // The minute map of the day: one 4-minute digit per character, hour 10 starting with the one minute recorded.
            string map;
            Assert.Equal(CGIFunction.Enum_QueryResult.OK, cgi.IsDataForMin(T0.Date.AddHours(23).AddMinutes(59), out map));
            string[] hours = map.Substring(map.IndexOf("min=") + 4).Split(';');
            Assert.Equal("1" + new string('0', 15), hours[10]);
            Assert.Equal(new string('0', 16), hours[9]);

            // The day's events, newest first, as the advanced backup lists them.
            List<CQEventData> events;
            cgi.GetEventDataOneDay(T0.Date.AddHours(23).AddMinutes(59).AddSeconds(59), out events, true);
            Assert.Equal(new[] { "PIR", "Motion" }, events.Select(x => x.Name));
            Assert.Equal(new[] { T0.AddSeconds(25), T0.AddSeconds(5) }, events.Select(x => x.Time));

            // The timeline's own listing hands each page to its handler.
            var pages = new List<string>();
            cgi.OnRefreshNewEvent += (list, date) => pages.AddRange(list);
            List<string> none;
            cgi.GetEventDataOneDay(T0, out none, true);
            Assert.Empty(none);
            Assert.Equal(2, pages.Count);
            Assert.StartsWith("PIR 1 2017/04/19 10:00:25", pages[0]);
        }

        [Fact]
        public void UnreachableRecorderGivesErrorWithItsException()
        {
            CGIFunction cgi = new CGIFunction() { IP = "127.0.0.1", Port = Recorder.FreePort() };
            List<DateTime> days;
            Assert.Equal(CGIFunction.Enum_QueryResult.Error, cgi.IsDataForDay(T0, "1", out days));
            Assert.Empty(days);
            Assert.NotNull(cgi.CGIError);
            bool hasdata;
            Assert.False(cgi.Test(T0, 0, out hasdata));
        }
    }
}
