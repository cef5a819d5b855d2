using System;
using System.Collections.Generic;
using System.Globalization;
using EagleEyesPlayback_Interop.SDK;
using Xunit;

namespace Playback.Tests
{
    /// <summary>
    /// The plain parts of 009's player: the download messages of EagleEyesPlayback.dll and its SYSTEMTIME.
    /// </summary>
    public class InteropTests
    {
        [Fact]
        public void DownloadMessageItemsAndTheSavedSnapshotsTime()
        {
            Dictionary<string, string> items = CQDownloadMessage.Parse("Percent=10; FileSaved=snap_86400_1.jpg;Bad;A=1=2\nPercent=40");
            Assert.Equal(new Dictionary<string, string>() { { "Percent", "40" }, { "FileSaved", "snap_86400_1.jpg" } }, items);
            Assert.Empty(CQDownloadMessage.Parse(null));

            DateTime time;
            Assert.True(CQDownloadMessage.TryGetFileTime(items["FileSaved"], out time));
            Assert.Equal(new DateTime(1970, 1, 2), time);
            Assert.False(CQDownloadMessage.TryGetFileTime("snapshot.jpg", out time));
        }

        [Fact]
        public void SystemTimeKeepsSecondsOnlyWhenAskedAndReadsBack()
        {
            DateTime t = new DateTime(2024, 5, 6, 7, 8, 9, 500);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0), new SYSTEMTIME(t).ToDateTime());
            SYSTEMTIME st = new SYSTEMTIME(t, true);
            Assert.Equal((short)DayOfWeek.Monday, st.DayOfWeek);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), st.ToDateTime());
            // The player reads the frame's time back from ToString1.
            Assert.Equal(st.ToDateTime(), DateTime.Parse(st.ToString1(), CultureInfo.InvariantCulture));
            Assert.Throws<ArgumentOutOfRangeException>(() => new SYSTEMTIME().ToDateTime());
        }
    }
}
